/*
 * Shows a modal progress overlay while AsyncIndexedDbService initializes the browser database or
 * stores a batch of items. A caller holding a reference to the component calls
 * InitializeDatabaseAsync or StoreDataAsync and awaits the bool result. Each call makes the
 * overlay visible and builds a Progress<string> whose callback copies each message into
 * ProgressMessage, takes a percentage from "(NN%)" text into Progress, and re-renders. The overlay
 * hides when the service returns, or after a 2 second pause when the service throws. Cancel hides
 * it and raises OnCancel, and the token source it cancels is the one InitializeDatabaseAsync
 * checks before raising OnComplete.
 */
using Blazor.Services.Api;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System.Threading;

namespace Blazor.UI.RCL.Components.Common
{
    public class AsyncDatabaseLoader : ApplicationComponentBase
    {
        #region Injections

        [Inject]
        private ILogger<AsyncDatabaseLoader> Logger { get; set; } = default!;

        [Inject]
        private AsyncIndexedDbService AsyncIndexedDb { get; set; } = default!;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        [Inject]
        private IStringLocalizer<AppRes> localizer { get; set; } = default!;

        #endregion

        #region Parameters

        [Parameter]
        public string Title { get; set; } = "Loading Database";

        [Parameter]
        public string Description { get; set; } = "Please wait while we prepare your data...";

        [Parameter]
        public bool ShowCancelButton { get; set; } = true;

        [Parameter]
        public EventCallback OnCancel { get; set; }

        [Parameter]
        public EventCallback<bool> OnComplete { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// IsVisible toggles an inline display:none on the root rather than removing markup, so the
        /// tree keeps the same shape. Progress is used unclamped as a CSS width percentage.
        /// </summary>
        private bool IsVisible = false;
        private int Progress = 0;
        private string ProgressMessage = "";
        /// <summary>
        /// Created anew by each InitializeDatabaseAsync call and read only after the service
        /// returns; StoreDataAsync does not create one.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;

        /// <summary>
        /// Emitted as raw markup next to the loader on every render, including while hidden, so
        /// these class rules are in the page whenever the component is.
        /// </summary>
        private const string LoaderStyles =
            "<style>\r\n" +
            ".loader-overlay {\r\n" +
            "    position: fixed;\r\n" +
            "    top: 0;\r\n" +
            "    left: 0;\r\n" +
            "    width: 100%;\r\n" +
            "    height: 100%;\r\n" +
            "    background: rgba(0, 0, 0, 0.7);\r\n" +
            "    display: flex;\r\n" +
            "    align-items: center;\r\n" +
            "    justify-content: center;\r\n" +
            "    z-index: 9999;\r\n" +
            "}\r\n" +
            "\r\n" +
            ".loader-content {\r\n" +
            "    background: white;\r\n" +
            "    padding: 30px;\r\n" +
            "    border-radius: 12px;\r\n" +
            "    max-width: 400px;\r\n" +
            "    width: 90%;\r\n" +
            "    text-align: center;\r\n" +
            "    box-shadow: 0 8px 32px rgba(0, 0, 0, 0.3);\r\n" +
            "}\r\n" +
            "\r\n" +
            ".loader-header h3 {\r\n" +
            "    margin: 0 0 10px 0;\r\n" +
            "    color: #333;\r\n" +
            "}\r\n" +
            "\r\n" +
            ".loader-header p {\r\n" +
            "    margin: 0 0 20px 0;\r\n" +
            "    color: #666;\r\n" +
            "    font-size: 14px;\r\n" +
            "}\r\n" +
            "\r\n" +
            ".progress-container {\r\n" +
            "    margin: 20px 0;\r\n" +
            "}\r\n" +
            "\r\n" +
            ".progress-bar {\r\n" +
            "    width: 100%;\r\n" +
            "    height: 8px;\r\n" +
            "    background: #e0e0e0;\r\n" +
            "    border-radius: 4px;\r\n" +
            "    overflow: hidden;\r\n" +
            "    margin-bottom: 10px;\r\n" +
            "}\r\n" +
            "\r\n" +
            ".progress-fill {\r\n" +
            "    height: 100%;\r\n" +
            "    background: linear-gradient(90deg, #4CAF50, #45a049);\r\n" +
            "    transition: width 0.3s ease;\r\n" +
            "}\r\n" +
            "\r\n" +
            ".progress-text {\r\n" +
            "    font-size: 12px;\r\n" +
            "    color: #666;\r\n" +
            "}\r\n" +
            "\r\n" +
            ".cancel-button {\r\n" +
            "    background: #f44336;\r\n" +
            "    color: white;\r\n" +
            "    border: none;\r\n" +
            "    padding: 8px 16px;\r\n" +
            "    border-radius: 4px;\r\n" +
            "    cursor: pointer;\r\n" +
            "    margin-top: 15px;\r\n" +
            "}\r\n" +
            "\r\n" +
            ".cancel-button:hover {\r\n" +
            "    background: #d32f2f;\r\n" +
            "}\r\n" +
            "</style>";

        #endregion

        #region Rendering

        /// <summary>
        /// The style markup is a sibling after the root div, not inside it, so display:none on the
        /// root leaves it in place. The whitespace markup calls only add text nodes between
        /// elements.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "database-loader");
            builder.AddAttribute(2, "style", IsVisible ? "" : "display: none;");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "loader-overlay");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "loader-content");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "loader-header");
            builder.OpenElement(9, "h3");
            builder.AddContent(10, Title);
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n                ");
            builder.OpenElement(12, "p");
            builder.AddContent(13, Description);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(14, "\r\n            \r\n            ");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "progress-container");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "progress-bar");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "progress-fill");
            // Example: a Progress of 45 renders the style "width: 45%".
            builder.AddAttribute(21, "style", $"width: {Progress}%");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n                ");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "progress-text");
            builder.AddContent(25, ProgressMessage);
            builder.CloseElement();
            builder.CloseElement();

            // Shown by default. Without this button, the overlay stays up until the operation
            // finishes.
            if (ShowCancelButton)
            {
                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "class", "cancel-button");
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                builder.AddContent(29, "Cancel");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(30, "\r\n\r\n");
            builder.AddMarkupContent(31, LoaderStyles);
        }

        #endregion

        #region Public Methods

        /* Initializes IndexedDB with progress reporting */
        public async Task<bool> InitializeDatabaseAsync()
        {
            // The first StateHasChanged shows the overlay at 0% before the service call starts.
            IsVisible = true;
            Progress = 0;
            ProgressMessage = "Starting initialization...";
            StateHasChanged();

            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                var progressReporter = new Progress<string>(message =>
                {
                    // Progress<T> runs its handler on the synchronization context captured at
                    // construction or on the thread pool, so the update is wrapped in InvokeAsync
                    // to run on the component's dispatcher. The returned task is not awaited, so
                    // reporting does not wait for the render.
                    InvokeAsync(() =>
                    {
                        ProgressMessage = message;

                        /* Parse progress percentage from message */
                        if (message.Contains("(") && message.Contains("%)"))
                        {
                            // Example: "Writing records (45%)" puts startIndex just past the last
                            // '(' and endIndex at the last "%)", so the substring is "45" and
                            // Progress becomes 45. Text that is not an integer, such as "(4.5%)",
                            // fails TryParse and leaves Progress unchanged, while the message
                            // still updates.
                            var startIndex = message.LastIndexOf("(") + 1;
                            var endIndex = message.LastIndexOf("%)");
                            if (int.TryParse(message.Substring(startIndex, endIndex - startIndex), out int progressValue))
                            {
                                Progress = progressValue;
                            }
                        }

                        StateHasChanged();
                    });
                });

                // OnComplete is raised on success with the service result and on failure with
                // false. After a Cancel the parent has had OnCancel, so OnComplete is not raised.
                var result = await AsyncIndexedDb.InitializeWithUserConsentAsync(progressReporter);

                // The overlay is hidden before the parent hears about completion.
                IsVisible = false;
                StateHasChanged();
                if (!_cancellationTokenSource.IsCancellationRequested)
                    await OnComplete.InvokeAsync(result);
                return result;
            }
            catch (Exception ex)
            {
                // The failure path keeps the overlay 2000 ms before hiding it, then reports false
                // both through OnComplete and through the return value.
                Logger.LogError(ex, "Database initialization failed");
                ProgressMessage = "Initialization failed";
                await Task.Delay(2000);
                IsVisible = false;
                StateHasChanged();
                await OnComplete.InvokeAsync(false);
                return false;
            }
        }

        /* Stores data with progress reporting */
        public async Task<bool> StoreDataAsync<T>(IEnumerable<T> data, string operationTitle = "Storing Data")
        {
            // Title is a parameter assigned directly here, so a later parameter update from the
            // parent replaces it. Unlike InitializeDatabaseAsync, this method raises no OnComplete
            // and creates no token source; the caller only receives the returned bool.
            Title = operationTitle;
            IsVisible = true;
            Progress = 0;
            ProgressMessage = "Preparing data...";
            StateHasChanged();

            try
            {
                var progressReporter = new Progress<string>(message =>
                {
                    InvokeAsync(() =>
                    {
                        ProgressMessage = message;

                        /* Parse progress percentage from message */
                        if (message.Contains("(") && message.Contains("%)"))
                        {
                            var startIndex = message.LastIndexOf("(") + 1;
                            var endIndex = message.LastIndexOf("%)");
                            if (int.TryParse(message.Substring(startIndex, endIndex - startIndex), out int progressValue))
                            {
                                Progress = progressValue;
                            }
                        }

                        StateHasChanged();
                    });
                });

                var result = await AsyncIndexedDb.StoreDataAsync(data, progressReporter);

                IsVisible = false;
                StateHasChanged();
                return result;
            }
            catch (Exception ex)
            {
                // On failure the overlay stays up 2000 ms, then hides, and false is returned.
                Logger.LogError(ex, "Data storage failed");
                ProgressMessage = "Storage failed";
                await Task.Delay(2000);
                IsVisible = false;
                StateHasChanged();
                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// _cancellationTokenSource is null until the first InitializeDatabaseAsync, which is why
        /// the call is null-conditional. The overlay hides at once and OnCancel is raised.
        /// </summary>
        private async Task Cancel()
        {
            _cancellationTokenSource?.Cancel();
            IsVisible = false;
            StateHasChanged();
            await OnCancel.InvokeAsync();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes the source left by the latest initialization, if any.
        /// </summary>
        public void Dispose()
        {
            _cancellationTokenSource?.Dispose();
        }

        #endregion
    }
}

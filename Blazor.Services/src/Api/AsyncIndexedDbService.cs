/*
 * Wraps browser IndexedDB storage behind JavaScript interop calls. A successful initialization
 * sets an in-memory flag, and StoreDataAsync refuses to store until that flag is set, so
 * initialization must come first. Data is serialized to JSON in .NET and handed to script as one
 * string. Script-side progress comes back through a ProgressCallback wrapped in a
 * DotNetObjectReference, which forwards it to the caller's optional IProgress. Interop errors are
 * caught and turned into a false result, and where a progress sink exists the error message is
 * reported to it.
 */
using Microsoft.JSInterop;
using System.Text.Json;

namespace Blazor.Services.Api
{
    public class AsyncIndexedDbService
    {
        private readonly IJSRuntime _jsRuntime;
        /// <summary>
        /// Set only from the script's initialization result; it stays false after a failed or
        /// thrown attempt, so later stores are refused.
        /// </summary>
        private bool _isInitialized;

        public AsyncIndexedDbService(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        /// <summary>
        /// Initialize the database only if the user has granted storage permission
        /// </summary>
        public async Task<bool> InitializeWithUserConsentAsync(IProgress<string>? progress = null)
        {
            try
            {
                progress?.Report("Initializing database...");

                // The script receives a reference it can call back into
                // ProgressCallback.ReportProgress while it works; with a null progress the
                // callbacks do nothing.
                var result = await _jsRuntime.InvokeAsync<bool>(
                    "asyncIndexedDb.initializeAsync",
                    DotNetObjectReference.Create(new ProgressCallback(progress)));

                _isInitialized = result;
                return result;
            }
            catch (Exception ex)
            {
                progress?.Report($"Initialization failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Serialize data to JSON and store it in the database
        /// </summary>
        public async Task<bool> StoreDataAsync<T>(IEnumerable<T> data, IProgress<string>? progress = null)
        {
            if (!_isInitialized)
            {
                progress?.Report("Database not initialized");
                return false;
            }

            try
            {
                // Serializing here means the script sees a JSON string rather than marshalled
                // objects; a serialization exception falls into the catch below and returns false.
                var jsonData = JsonSerializer.Serialize(data);
                
                return await _jsRuntime.InvokeAsync<bool>(
                    "asyncIndexedDb.storeDataAsync",
                    jsonData,
                    DotNetObjectReference.Create(new ProgressCallback(progress)));
            }
            catch (Exception ex)
            {
                progress?.Report($"Storage failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Check if storage permission is available
        /// </summary>
        public async Task<bool> CheckStoragePermissionAsync()
        {
            try
            {
                // Any interop failure, such as the script not being loaded, is treated the same as
                // having no consent.
                return await _jsRuntime.InvokeAsync<bool>("asyncIndexedDb.hasUserConsent");
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Helper class for JavaScript progress callbacks
    /// </summary>
    public class ProgressCallback
    {
        private readonly IProgress<string>? _progress;

        public ProgressCallback(IProgress<string>? progress)
        {
            _progress = progress;
        }

        [JSInvokable]
        public void ReportProgress(string message, int percentage)
        {
            _progress?.Report($"{message} ({percentage}%)");
        }
    }
}

/*
 * Opens directory and file pickers in Blazor by calling functions in a JavaScript module imported
 * from ./js/fileInterop.js. The import runs once, on the first picker call that reaches it, and
 * later calls await the same task. Without a JS runtime no module task is created and the pickers
 * return null. Any exception inside a picker is written to the console and also gives null.
 * DisposeAsync releases the module only if the import was started.
 */
using System;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using Blazor.Services.View.Logic.Interfaces;

namespace Blazor.Services.View.Logic
{
    public class FileInteropService : IFileInteropService, IAsyncDisposable
    {
        /// <summary>
        /// Lazy defers the import until a picker first needs it and shares one import task across
        /// all calls; it stays null when no runtime was given.
        /// </summary>
        private readonly Lazy<Task<IJSObjectReference>>? _moduleTask;
        private readonly IJSRuntime _jsRuntime;

        public FileInteropService(IJSRuntime? jsRuntime = null)
        {
            // The null-forgiving operator only silences the compiler; the field can still be null
            // and PickDirectoryAsync checks for it.
            _jsRuntime = jsRuntime!;
            if (jsRuntime != null)
            {
                _moduleTask = new(() => jsRuntime.InvokeAsync<IJSObjectReference>(
                    "import", "./js/fileInterop.js").AsTask());
            }
        }

        public async Task<string?> PickDirectoryAsync(string? startingDirectory = null)
        {
            try
            {
                if (_jsRuntime == null || _moduleTask == null)
                {
                    // No JS runtime available: no picker
                    return null;
                }
                
                // Client-side: use JS file picker
                var module = await _moduleTask.Value;
                return await module.InvokeAsync<string?>("pickDirectory", startingDirectory);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in PickDirectoryAsync: {ex.Message}");
                return null;
            }
        }

        public async Task<string?> PickFileAsync(string? filters = null)
        {
            try
            {
                // Checking only the module task is enough here, because it is null exactly when no
                // runtime was passed in.
                if (_moduleTask == null)
                {
                    return null;
                }
                
                var module = await _moduleTask.Value;
                return await module.InvokeAsync<string?>("pickFile", filters);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in PickFileAsync: {ex.Message}");
                return null;
            }
        }

        public async Task<string?> PickSaveFileAsync(string suggestedName, string? filters = null)
        {
            try
            {
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in PickSaveFileAsync: {ex.Message}");
                return null;
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Checking IsValueCreated avoids starting an import just to dispose it when no picker
            // was ever used.
            if (_moduleTask?.IsValueCreated is true)
            {
                try
                {
                    var module = await _moduleTask.Value;
                    // A disconnected circuit during this call is ignored; other exceptions
                    // propagate to the caller of DisposeAsync.
                    await module.DisposeAsync();
                }
                catch (JSDisconnectedException)
                {
                    // Ignore disposal errors for disconnected circuits
                }
            }
        }
    }
}

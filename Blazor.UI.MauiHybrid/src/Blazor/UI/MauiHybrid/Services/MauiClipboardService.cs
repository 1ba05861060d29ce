using Blazor.UI.RCL.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Blazor.UI.MauiHybrid.Services;

/// <summary>
/// Copies text to the platform clipboard through the native API.
///
/// The write is marshalled onto the main thread, and the result is read back
/// a few times to verify that the clipboard actually holds the copied text.
/// </summary>
public sealed class MauiClipboardService : IClipboardService
{
    private const int VerificationAttempts = 3;

    public async Task SetTextAsync(string text)
    {
        // Null is treated as empty text, so the read-back comparison always has a non-null target.
        var normalizedText = text ?? string.Empty;
        await MainThread.InvokeOnMainThreadAsync(() =>
            Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(normalizedText));

        // A write can return without the clipboard holding the text, so the result is checked
        // before reporting success.
        if (await ClipboardMatchesAsync(normalizedText))
            return;

        throw new InvalidOperationException(
            "Clipboard could not be updated on this device.");
    }

    public async Task<string> GetTextAsync()
    {
        return await MainThread.InvokeOnMainThreadAsync(() =>
            Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.GetTextAsync());
    }

    private static async Task<bool> ClipboardMatchesAsync(string expectedText)
    {
        // Up to three reads 40 ms apart, about 120 ms at most, before giving up.
        for (var attempt = 0; attempt < VerificationAttempts; attempt++)
        {
            var actualText = await MainThread.InvokeOnMainThreadAsync(() =>
                Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.GetTextAsync()) ?? string.Empty;
            // Ordinal comparison requires an exact character match, with no case or culture
            // folding.
            if (string.Equals(actualText, expectedText, StringComparison.Ordinal))
                return true;

            await Task.Delay(40);
        }

        return false;
    }
}

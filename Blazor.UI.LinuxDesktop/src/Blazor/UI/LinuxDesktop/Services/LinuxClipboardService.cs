/*
 * Copies and pastes clipboard text through external commands, trying the Wayland tool first and
 * then two X11 tools.
 */
using System;
using System.Threading.Tasks;

namespace Blazor.UI.LinuxDesktop.Services;

public sealed class LinuxClipboardService : RCL.Services.IClipboardService
{
    public async Task SetTextAsync(string text)
    {
        // Any non-null result, even an empty string, counts as success and stops the search.
        if (await LinuxProcess.TryReadAsync("wl-copy", string.Empty, text) is not null)
        {
            return;
        }

        if (await LinuxProcess.TryReadAsync("xclip", "-selection clipboard", text) is not null)
        {
            return;
        }

        if (await LinuxProcess.TryReadAsync("xsel", "--clipboard --input", text) is not null)
        {
            return;
        }

        throw new InvalidOperationException("No Linux clipboard command was available. Install wl-clipboard, xclip, or xsel.");
    }

    /// <summary>
    /// Returns null when all three commands yield null, whereas SetTextAsync throws in that case.
    /// </summary>
    public async Task<string?> GetTextAsync()
    {
        var text = await LinuxProcess.TryReadAsync("wl-paste", "--no-newline");
        text ??= await LinuxProcess.TryReadAsync("xclip", "-selection clipboard -o");
        text ??= await LinuxProcess.TryReadAsync("xsel", "--clipboard --output");
        return text;
    }
}

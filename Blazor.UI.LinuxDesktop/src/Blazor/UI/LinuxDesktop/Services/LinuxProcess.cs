using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace Blazor.UI.LinuxDesktop.Services;

/// <summary>
/// Runs the desktop's command-line tools (clipboard, file dialogs, xdg-open). A tool that is not
/// installed counts as a failure, never as an exception.
/// </summary>
internal static class LinuxProcess
{
    /// <summary>
    /// Runs the tool and waits for it. With input, the text is written to its standard input and
    /// an empty string means success; without, its output is returned less one trailing newline.
    /// Null when the tool is missing or exits with a non-zero code (a cancelled dialog does).
    /// </summary>
    public static async Task<string?> TryReadAsync(string fileName, string arguments, string? input = null)
    {
        var startInfo = new ProcessStartInfo(fileName, arguments)
        {
            UseShellExecute = false,
            RedirectStandardInput = input is not null,
            // A clipboard owner such as xclip stays in the background holding the selection; had it
            // our output pipe, reading to its end would wait until it exits.
            RedirectStandardOutput = input is null,
            StandardOutputEncoding = input is null ? Encoding.UTF8 : null,
        };

        Process? process;
        try
        {
            process = Process.Start(startInfo);
        }
        catch (Win32Exception)
        {
            return null;
        }

        if (process is null)
        {
            return null;
        }

        using (process)
        {
            var output = string.Empty;
            if (input is not null)
            {
                await process.StandardInput.WriteAsync(input);
                process.StandardInput.Close();
            }
            else
            {
                output = await process.StandardOutput.ReadToEndAsync();
            }

            await process.WaitForExitAsync();
            if (process.ExitCode != 0)
            {
                return null;
            }

            return output.EndsWith('\n') ? output[..^1] : output;
        }
    }

    /// <summary>
    /// Starts the tool without waiting for it; true when it could be started.
    /// </summary>
    public static Task<bool> TryStartAsync(string fileName, string arguments)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
            return Task.FromResult(process is not null);
        }
        catch (Win32Exception)
        {
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Quotes one argument for ProcessStartInfo.Arguments, whose parser splits on spaces and reads
    /// double quotes and the backslashes before them as escapes.
    /// </summary>
    public static string Quote(string value)
    {
        var builder = new StringBuilder("\"");
        var backslashes = 0;
        foreach (var character in value)
        {
            if (character == '\\')
            {
                backslashes++;
                continue;
            }

            // Backslashes before a quote are doubled and the quote escaped; elsewhere they stay as
            // they are.
            builder.Append('\\', character == '"' ? backslashes * 2 + 1 : backslashes);
            builder.Append(character);
            backslashes = 0;
        }

        // Backslashes before the closing quote are doubled so they do not escape it.
        builder.Append('\\', backslashes * 2);
        return builder.Append('"').ToString();
    }
}

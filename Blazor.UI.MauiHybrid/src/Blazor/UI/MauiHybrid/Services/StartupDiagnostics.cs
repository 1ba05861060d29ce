using System.Diagnostics;

namespace Blazor.UI.MauiHybrid.Services;

/// <summary>
/// Startup log of the MAUI head. Each entry is a timestamped line appended to
/// startup-diagnostics.log in the app data directory, the file that
/// MauiStartupDiagnosticsFileService reads and exports, so a start that fails before the first
/// page renders can still be traced. Logging never throws: an entry that cannot be written
/// still goes to the debug output.
/// </summary>
public static class StartupDiagnostics
{
    private const string LogFileName = "startup-diagnostics.log";
    private static readonly object Gate = new();
    private static bool _globalExceptionLoggingInitialized;

    /// <summary>
    /// Logs unhandled exceptions of the app domain and unobserved task exceptions; only the first
    /// call subscribes.
    /// </summary>
    public static void InitializeGlobalExceptionLogging()
    {
        lock (Gate)
        {
            if (_globalExceptionLoggingInitialized)
            {
                return;
            }

            _globalExceptionLoggingInitialized = true;
        }

        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            if (e.ExceptionObject is Exception exception)
            {
                Log(exception, $"Unhandled exception (terminating={e.IsTerminating})");
            }
            else
            {
                Log($"Unhandled exception object (terminating={e.IsTerminating}): {e.ExceptionObject}");
            }
        };
        TaskScheduler.UnobservedTaskException += (_, e) => Log(e.Exception, "Unobserved task exception");
    }

    public static void Log(string message)
    {
        Write($"{DateTimeOffset.Now:O} {message}");
    }

    public static void Log(Exception exception, string message)
    {
        Write($"{DateTimeOffset.Now:O} {message}{Environment.NewLine}{exception}");
    }

    private static void Write(string entry)
    {
        Debug.WriteLine(entry);
        try
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, LogFileName);
            lock (Gate)
            {
                File.AppendAllText(path, entry + Environment.NewLine);
            }
        }
        catch (Exception)
        {
            // The log must not break the start it records; the entry went to the debug output.
        }
    }
}

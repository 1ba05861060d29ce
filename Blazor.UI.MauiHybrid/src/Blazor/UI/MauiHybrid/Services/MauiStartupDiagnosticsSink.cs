/*
 * Forwards each startup message, with or without an exception, to the static StartupDiagnostics
 * logger.
 */
using Blazor.UI.RCL.Services.Diagnostics;

namespace Blazor.UI.MauiHybrid.Services;

public sealed class MauiStartupDiagnosticsSink : IStartupDiagnosticsSink
{
    public void Log(string message)
    {
        StartupDiagnostics.Log(message);
    }

    public void Log(Exception exception, string message)
    {
        StartupDiagnostics.Log(exception, message);
    }
}

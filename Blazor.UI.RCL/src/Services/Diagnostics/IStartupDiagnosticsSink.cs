namespace Blazor.UI.RCL.Services.Diagnostics;

/// <summary>
/// Receives startup diagnostic messages from platform hosts.  Mobile and
/// desktop implementations persist the messages locally so crashes that occur
/// before <c>MainPage</c> renders remain recoverable; web can leave this
/// unbound because DevTools already capture the browser console.
/// </summary>
public interface IStartupDiagnosticsSink
{
    /// <summary>
    /// Web leaves this sink unbound, so shared code must resolve it as optional before logging.
    /// </summary>
    void Log(string message);
    void Log(Exception exception, string message);
}

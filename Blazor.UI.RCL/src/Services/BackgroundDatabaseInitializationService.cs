namespace Blazor.UI.RCL.Services;

/// <summary>
/// State of the background set-up of the offline deep-sky database, read by the search page to
/// tell "still downloading" apart from "not downloaded".
/// </summary>
public class BackgroundDatabaseInitializationService
{
    /// <summary>
    /// True while a background set-up runs; nothing in this app starts one yet, so it stays false.
    /// </summary>
    public bool IsInitializing { get; private set; }
}

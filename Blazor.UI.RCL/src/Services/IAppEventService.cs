namespace Blazor.UI.RCL.Services
{
    /// <summary>
    /// Local application events: one part of the app announces something (e.g. "mosaic" /
    /// "mosaic_image_selected") and the parts listening act on it.
    /// </summary>
    public interface IAppEventService
    {
        event Func<string, string, string, object?, Task>? EventFired;

        Task FireEventAsync(string source, string eventName, string value, object? payload);
    }
}

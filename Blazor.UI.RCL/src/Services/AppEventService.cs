/*
 * Raises the app-wide event by awaiting its listeners one at a time, in subscription order.
 */
namespace Blazor.UI.RCL.Services
{
    public class AppEventService : IAppEventService
    {
        public event Func<string, string, string, object?, Task>? EventFired;

        /// <summary>Calls every listener in turn and waits for each.</summary>
        public async Task FireEventAsync(string source, string eventName, string value, object? payload)
        {
            if (EventFired is null)
            {
                return;
            }

            // If a listener throws, the loop ends: later listeners are not called and the
            // exception reaches the caller.
            foreach (var listener in EventFired.GetInvocationList().Cast<Func<string, string, string, object?, Task>>())
            {
                await listener(source, eventName, value, payload);
            }
        }
    }
}

/*
 * Shows each remote client's status on a dashboard: the list is loaded once over REST and then
 * kept current by SignalR pushes. On start-up both push handlers are attached, the connection
 * opens, and then the REST list is fetched. A full-list push merges into the shared `_clients`
 * list and drops clients it no longer reports, while a single-client push merges one entry. Every
 * push-driven change runs through InvokeAsync. The remaining helpers turn a client's state and
 * weather readings into CSS classes, an icon, a 0–100 score and a tooltip for the markup.
 */
using Blazor.Services.Core.Scheduler;
using Blazor.Services.Api.Client;
using Blazor.Services.Api.Client.Interfaces;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Client;

namespace Blazor.UI.RCL.Components.Dashboard;

public partial class ClientStatusWidget : ApplicationComponentBase, IAsyncDisposable
{
    [Inject]
    private NavigationManager Navigation { get; set; } = null!;
    [Inject]
    private SchedulerDashboardStateService DashboardStateService { get; set; } = null!;
    [Inject]
    private IClientStatusSignalRService SignalRService { get; set; } = null!;
    [Inject]
    private IRemoteCommandApiService CommandService { get; set; } = null!;
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = null!;

    private List<ClientStatusDto>? _clients;
    private bool _isLoading = true;

    protected override async Task OnInitializedAsync()
    {
        // The handlers are already attached when ConnectAsync runs, so pushes that arrive during
        // or right after connecting are handled.
        SignalRService.OnAllClientStatusesUpdated += OnStatusesUpdated;
        SignalRService.OnClientStatusUpdated += OnStatusUpdated;

        await SignalRService.ConnectAsync();
        await LoadClientsAsync();
    }

    private async Task LoadClientsAsync()
    {
        // Re-render before the request so the component shows `_isLoading` as true while the call
        // is awaited.
        _isLoading = true;
        StateHasChanged();

        try
        {
            _clients = await CommandService.GetClientsStatusAsync();
        }
        catch
        {
            // Any failure leaves an empty list rather than null, so loading still ends. A later
            // full push then takes the empty-list branch and adopts the pushed list as-is.
            _clients = new();
        }
        finally
        {
            _isLoading = false;
            StateHasChanged();
        }
    }

    private void OnStatusesUpdated(List<ClientStatusDto> statuses) => InvokeAsync(() =>
    {
        if (_clients == null || !_clients.Any())
        {
            // No REST data arrived before the first SignalR push — use SignalR data as-is.
            _clients = statuses;
        }
        else
        {
            // Merge incoming SignalR data into the existing REST list instead of replacing it.
            foreach (var incoming in statuses)
                MergeOrAddClient(incoming);

            // Remove clients that are no longer reported by SignalR.
            var incomingIds = statuses.Select(s => s.ClientLicenseId).ToHashSet();
            // For example, if the list holds A, B and C and a push carries A and C, then A and C
            // are merged in place and B is removed.
            _clients.RemoveAll(c => !incomingIds.Contains(c.ClientLicenseId));
        }

        // Push handlers run outside the renderer's synchronization context, so the whole update,
        // including the re-render, is marshalled through InvokeAsync. The returned task is not awaited.
        StateHasChanged();
    });

    private void OnStatusUpdated(ClientStatusDto status) => InvokeAsync(() =>
    {
        // A single-client push that arrives before any list exists is ignored. An empty but
        // non-null list does accept the client through MergeOrAddClient.
        if (_clients == null) return;
        MergeOrAddClient(status);
        StateHasChanged();
    });

    /// <summary>
    /// Merges an incoming status into an existing list entry in-place, or appends it if the client is new.
    ///
    /// Merge logic is delegated to <see cref="SchedulerDashboardStateService.MergeClientStatus"/>.
    /// Plain-name fields (<c>ClientName</c>, <c>MachineName</c>) are then filled from the
    /// incoming snapshot when the existing entry has none and the incoming one is non-empty.
    /// </summary>
    private void MergeOrAddClient(ClientStatusDto status)
    {
        // With no list yet, a new list is started that holds only this entry.
        if (_clients == null) { _clients = new() { status }; return; }

        // Clients are matched by ClientLicenseId, and only the first match is updated.
        var existing = _clients.FirstOrDefault(c => c.ClientLicenseId == status.ClientLicenseId);
        if (existing is not null)
        {
            DashboardStateService.MergeClientStatus(existing, status);
            if (string.IsNullOrWhiteSpace(existing.ClientName) && !string.IsNullOrWhiteSpace(status.ClientName))
                existing.ClientName = status.ClientName;
            if (string.IsNullOrWhiteSpace(existing.MachineName) && !string.IsNullOrWhiteSpace(status.MachineName))
                existing.MachineName = status.MachineName;
        }
        else
        {
            _clients.Add(status);
        }
    }

    private void OpenRemoteControl(Guid clientId)
    {
        // The client id is passed as a query parameter. A Guid's default text form is hex digits
        // and hyphens only, so it needs no escaping.
        Navigation.NavigateTo($"/remote-control?clientId={clientId}");
    }

    /// <summary>
    /// Matching ignores case through ToLowerInvariant. A null state gives null and falls through to
    /// the default gray, the same as "idle".
    /// </summary>
    private string GetStateClass(string state) => state?.ToLowerInvariant() switch
    {
        "imaging" or "exposing" => "bg-green-100 text-green-800 dark:bg-green-900/50 dark:text-green-300",
        "idle" => "bg-gray-100 text-gray-600 dark:bg-gray-600 dark:text-gray-300",
        "slewing" or "centering" => "bg-orange-100 text-orange-800 dark:bg-orange-900/50 dark:text-orange-300",
        "parking" or "parked" => "bg-yellow-100 text-yellow-800 dark:bg-yellow-900/50 dark:text-yellow-300",
        "autofocusing" => "bg-purple-100 text-purple-800 dark:bg-purple-900/50 dark:text-purple-300",
        "error" => "bg-red-100 text-red-800 dark:bg-red-900/50 dark:text-red-300",
        _ => "bg-gray-100 text-gray-600 dark:bg-gray-600 dark:text-gray-300"
    };

    private int GetWeatherScore(ClientStatusDto client)
    {
        // Each penalty is truncated to an int separately. For example, cloud 40, humidity 90 and
        // wind 25 give 100 − 20 − 15 − 10 = 55.
        var score = 100;
        
        // Cloud cover penalty
        if (client.WeatherCloudCover.HasValue)
            score -= (int)(client.WeatherCloudCover.Value * 0.5);
        
        // Humidity penalty (above 80% is bad)
        if (client.WeatherHumidity.HasValue && client.WeatherHumidity > 80)
            score -= (int)((client.WeatherHumidity.Value - 80) * 1.5);
        
        // Wind speed penalty (above 20 km/h is bad)
        if (client.WeatherWindSpeed.HasValue && client.WeatherWindSpeed > 20)
            score -= (int)((client.WeatherWindSpeed.Value - 20) * 2);
        
        // Heavy readings can push the score below zero, which the clamp raises to 0. For example,
        // cloud 100, humidity 100 and wind 40 give −20, which becomes 0.
        return Math.Clamp(score, 0, 100);
    }

    private string GetWeatherIconSvg(ClientStatusDto client)
    {
        // The 70 threshold matches GetWeatherScoreClass, so a cloud icon always comes with red or
        // yellow text.
        var score = GetWeatherScore(client);

        // Cloudy (score < 70): cloud icon
        if (score < 70)
        {
            return "<svg viewBox=\"0 0 24 24\" width=\"14\" height=\"14\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M17.5 19H8a5 5 0 1 1 1.4-9.8A6 6 0 0 1 21 11.5 3.5 3.5 0 0 1 17.5 19Z\"/></svg>";
        }

        // Clear/good (score >= 70): sun icon
        return "<svg viewBox=\"0 0 24 24\" width=\"14\" height=\"14\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><circle cx=\"12\" cy=\"12\" r=\"4\"/><path d=\"M12 2v2M12 20v2M4.93 4.93l1.41 1.41M17.66 17.66l1.41 1.41M2 12h2M20 12h2M4.93 19.07l1.41-1.41M17.66 6.34l1.41-1.41\"/></svg>";
    }

    private string GetWeatherScoreClass(ClientStatusDto client)
    {
        var score = GetWeatherScore(client);
        
        // There are three bands: below 40 is red, 40–69 is yellow, and 70 or above is green. For
        // example, a score of 55 is yellow.
        if (score < 70)  // Cloudy: red/yellow
            return score < 40 ? "text-red-600 dark:text-red-400" : "text-yellow-600 dark:text-yellow-400";
        else  // Good/sunny: green
            return "text-green-600 dark:text-green-400";
    }

    private string GetWeatherTooltip(ClientStatusDto client)
    {
        // Only the readings that are present are listed. Wind lowers the score but is never shown
        // here.
        var details = new List<string>();
        if (client.WeatherCloudCover.HasValue)
            details.Add($"Cloud: {client.WeatherCloudCover:F0}%");
        if (client.WeatherHumidity.HasValue)
            details.Add($"Humidity: {client.WeatherHumidity:F0}%");
        if (client.WeatherTemperature.HasValue)
            details.Add($"Temp: {client.WeatherTemperature:F1}°C");
        // The score is always appended last. A client with no readings therefore gets just "Score:
        // 100/100".
        details.Add($"Score: {GetWeatherScore(client)}/100");
        
        return string.Join(", ", details);
    }

    public async ValueTask DisposeAsync()
    {
        // The handlers are detached before disconnecting, so no further pushes reach this
        // component.
        SignalRService.OnAllClientStatusesUpdated -= OnStatusesUpdated;
        SignalRService.OnClientStatusUpdated -= OnStatusUpdated;
        await SignalRService.DisconnectAsync();
    }
}

/*
 * Registers and removes push-notification devices through the backend. Both calls return the
 * device registration list the server sends back after the change. They share one response reader
 * that deserializes the stream with camel-case, case-insensitive options and turns a JSON null
 * into an empty list. Arguments are validated before any request is made. HTTP, JSON and
 * unsupported-content errors are logged with the device id and rethrown unchanged.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Blazor.Services.Api.AUser.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Notifications;

namespace Blazor.Services.Api.AUser;

public class PushDeviceApiService : IPushDeviceApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<PushDeviceApiService> _logger;
    /// <summary>
    /// Unlike the notification client, these options have no string enum converter.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public PushDeviceApiService(HttpClient httpClient, ILogger<PushDeviceApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<IReadOnlyList<PushDeviceRegistrationDto>> RegisterDeviceAsync(
        RegisterPushDeviceRequestDto request,
        CancellationToken cancellationToken = default)
    {
        // This check is outside the try, so a null request throws ArgumentNullException without
        // logging.
        ArgumentNullException.ThrowIfNull(request);

        try
        {
            var response = await _httpClient.PostAsJsonAsync(
                "api/push/devices/register",
                request,
                cancellationToken);
            response.EnsureSuccessStatusCode();

            // Both calls pass their token on, so cancellation also stops reading the response.
            return await ReadRegistrationsAsync(response, cancellationToken);
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException or NotSupportedException)
        {
            // The filter limits logging to HTTP, JSON and content-type failures. Cancellation and
            // other exceptions pass through unlogged.
            _logger.LogError(ex, "Failed to register push device {DeviceId}", request.DeviceId);
            throw;
        }
    }

    public async Task<IReadOnlyList<PushDeviceRegistrationDto>> RemoveDeviceAsync(
        string deviceId,
        CancellationToken cancellationToken = default)
    {
        // Null, empty or whitespace ids throw before any request is sent.
        ArgumentException.ThrowIfNullOrWhiteSpace(deviceId);

        try
        {
            // The id is escaped because it goes into a path segment. An id containing "/" or "?"
            // would otherwise change the route.
            var response = await _httpClient.DeleteAsync(
                $"api/push/devices/{Uri.EscapeDataString(deviceId)}",
                cancellationToken);
            response.EnsureSuccessStatusCode();

            return await ReadRegistrationsAsync(response, cancellationToken);
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException or NotSupportedException)
        {
            _logger.LogError(ex, "Failed to remove push device {DeviceId}", deviceId);
            throw;
        }
    }

    private async Task<IReadOnlyList<PushDeviceRegistrationDto>> ReadRegistrationsAsync(
        HttpResponseMessage response,
        CancellationToken cancellationToken)
    {
        // await using disposes the response stream once deserialization finishes or fails.
        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        var registrations = await JsonSerializer.DeserializeAsync<IReadOnlyList<PushDeviceRegistrationDto>>(
            stream,
            _jsonOptions,
            cancellationToken);

        // A JSON null body becomes an empty list, so both public methods never return null on
        // success.
        return registrations ?? Array.Empty<PushDeviceRegistrationDto>();
    }
}

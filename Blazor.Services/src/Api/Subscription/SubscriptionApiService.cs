/*
 * Calls the subscription endpoints: the user's subscription, the plan lists, and the checkout,
 * billing portal and client slot operations. Each public method starts its HTTP call and hands the
 * pending task to ReadAsync. ReadAsync awaits the call and deserializes the body on success. A
 * failed status or an HttpRequestException is logged and reaches callers as null rather than as an
 * exception.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Users;

namespace Blazor.Services.Api.Subscription;

/// <summary>
/// API service for the user's subscription and the plans on the "WebAPI" client. What the server
/// answers is passed on as it is; a failed call gives null.
/// </summary>
public class SubscriptionApiService : ISubscriptionApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SubscriptionApiService> _logger;
    private const string BaseUrl = "api/subscription";

    public SubscriptionApiService(HttpClient httpClient, ILogger<SubscriptionApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public Task<UserSubscriptionDto?> GetSubscriptionAsync() => ReadAsync<UserSubscriptionDto>(_httpClient.GetAsync(BaseUrl), "get subscription");

    /// <inheritdoc/>
    public Task<List<SubscriptionPlanDto>?> GetPlansAsync() => ReadAsync<List<SubscriptionPlanDto>>(_httpClient.GetAsync($"{BaseUrl}/plans"), "get plans");

    /// <inheritdoc/>
    public Task<List<SubscriptionPlanDto>?> GetCloudStoragePlansAsync() => ReadAsync<List<SubscriptionPlanDto>>(_httpClient.GetAsync($"{BaseUrl}/cloud-storage-plans"), "get cloud storage plans");

    /// <inheritdoc/>
    public Task<CreateCheckoutSessionResponse?> CreateCheckoutSessionAsync(string priceId, string successUrl, string cancelUrl, bool isOneTime = false, int quantity = 1) =>
        ReadAsync<CreateCheckoutSessionResponse>(_httpClient.PostAsJsonAsync($"{BaseUrl}/checkout", new { priceId, successUrl, cancelUrl, isOneTime, quantity }), "create checkout session");

    /// <inheritdoc/>
    public Task<CreatePortalSessionResponse?> CreatePortalSessionAsync(string returnUrl) =>
        ReadAsync<CreatePortalSessionResponse>(_httpClient.PostAsJsonAsync($"{BaseUrl}/portal", new { returnUrl }), "create portal session");

    /// <inheritdoc/>
    public Task<CreatePortalSessionResponse?> CreateClientSlotManagementSessionAsync(int desiredTotalClientSlots, string returnUrl) =>
        ReadAsync<CreatePortalSessionResponse>(_httpClient.PostAsJsonAsync($"{BaseUrl}/client-slots/portal", new { desiredTotalClientSlots, returnUrl }), "create client slot session");

    /// <inheritdoc/>
    public Task<UserSubscriptionDto?> UpdateClientSlotsAsync(int desiredTotalClientSlots) =>
        ReadAsync<UserSubscriptionDto>(_httpClient.PutAsJsonAsync($"{BaseUrl}/client-slots", new UpdateClientSlotsRequest { DesiredTotalClientSlots = desiredTotalClientSlots }), "update client slots");

    /// <inheritdoc/>
    public Task<CreateCheckoutSessionResponse?> CreateAdditionalClientCheckoutSessionAsync(int desiredTotalClientSlots, string interval, string successUrl, string cancelUrl) =>
        ReadAsync<CreateCheckoutSessionResponse>(_httpClient.PostAsJsonAsync($"{BaseUrl}/client-slots/checkout", new { desiredTotalClientSlots, interval, successUrl, cancelUrl }), "create client slot checkout");

    /// <summary>
    /// The request is already running when it is passed in, but it is awaited inside the try block,
    /// so an HttpRequestException it throws is still caught. action only labels the log entries. T
    /// is restricted to reference types so that null can stand for failure.
    /// </summary>
    private async Task<T?> ReadAsync<T>(Task<HttpResponseMessage> call, string action) where T : class
    {
        try
        {
            var response = await call;
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Subscription call '{Action}' failed with {StatusCode}", action, response.StatusCode);
                return null;
            }

            // A JSON null body also yields null, so null does not always mean a failed call;
            // deserialization exceptions are not caught here.
            return await response.Content.ReadFromJsonAsync<T>();
        }
        catch (HttpRequestException ex)
        {
            // Failures at the network level are logged with the exception and also answered with
            // null.
            _logger.LogError(ex, "Subscription call '{Action}' failed", action);
            return null;
        }
    }
}

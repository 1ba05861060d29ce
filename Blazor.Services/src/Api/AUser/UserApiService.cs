/*
 * Calls the users API over the injected HttpClient to load the signed-in user's base profile data
 * and to post updates to it. Each call reads the response body as text before checking the status.
 * On success it deserializes that text with Newtonsoft.Json into a UserBaseDTO. On failure it
 * turns the body into a readable message through ExtractApiErrorMessage, logs it with the status
 * code, and throws it as an ApplicationException.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Blazor.Services.Api.AUser.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Shared.Model.DTO.Users;

namespace Blazor.Services.Api.AUser;

public class UserApiService : IUserApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<UserApiService> _logger;

    public UserApiService(HttpClient httpClient, ILogger<UserApiService> logger)
    {
        _httpClient = httpClient;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<UserBaseDTO> GetUserBaseData()
    {
        // The relative path is resolved against the client's BaseAddress.
        var httpResponse = await _httpClient.GetAsync($"api/Users/auth");
        // Reading the body before the status check lets the same text feed either the error parser
        // or the deserializer.
        var content = await httpResponse.Content.ReadAsStringAsync();

        if (!httpResponse.IsSuccessStatusCode)
        {
            var errorMessage = ExtractApiErrorMessage(content, "Failed to load user profile data.");

            _logger.LogError(
                "Error loading user base data. Status: {StatusCode} {ReasonPhrase}. Response: {ResponseContent}",
                (int)httpResponse.StatusCode,
                httpResponse.ReasonPhrase ?? "Unknown",
                errorMessage);

            throw new ApplicationException(errorMessage);
        }

        // A body such as "null" deserializes to null, so callers get an empty DTO instead.
        return JsonConvert.DeserializeObject<UserBaseDTO>(content) ?? new UserBaseDTO();
    }

    public async Task<UserBaseDTO> UpdateUserBaseData(UserBaseDTO userBaseDTO)
    {
        // The route id comes from the DTO itself; the request body is written with
        // System.Net.Http.Json while the reply is read with Newtonsoft.Json.
        var httpResponse = await _httpClient.PostAsJsonAsync($"api/Users/{userBaseDTO.UserId}/basedata/update", userBaseDTO);
        var content = await httpResponse.Content.ReadAsStringAsync();

        if (!httpResponse.IsSuccessStatusCode)
        {
            var errorMessage = ExtractApiErrorMessage(content, "Failed to update user profile data.");

            _logger.LogError(
                "Error updating user base data. Status: {StatusCode} {ReasonPhrase}. Response: {ResponseContent}",
                (int)httpResponse.StatusCode,
                httpResponse.ReasonPhrase ?? "Unknown",
                errorMessage);

            throw new ApplicationException(errorMessage);
        }

        return JsonConvert.DeserializeObject<UserBaseDTO>(content) ?? new UserBaseDTO();
    }

    /// <summary>
    /// Tries, in order, a bare JSON string, the messages under "errors", then "detail", then
    /// "title", and falls back to the raw body.
    /// </summary>
    private static string ExtractApiErrorMessage(string content, string fallbackMessage)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return fallbackMessage;
        }

        try
        {
            using var document = JsonDocument.Parse(content);
            var root = document.RootElement;

            if (root.ValueKind == JsonValueKind.String)
            {
                var directValue = root.GetString();
                return string.IsNullOrWhiteSpace(directValue) ? fallbackMessage : directValue;
            }

            // For {"errors":{"Email":["Invalid."],"Name":["Required."]}} each property's array is
            // flattened in document order, giving "Invalid. Required."
            if (root.TryGetProperty("errors", out var errorsElement) && errorsElement.ValueKind == JsonValueKind.Object)
            {
                var messages = new List<string>();

                foreach (var errorProperty in errorsElement.EnumerateObject())
                {
                    var propertyErrors = errorProperty.Value;

                    foreach (var item in propertyErrors.EnumerateArray())
                    {
                        var text = item.GetString();
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            messages.Add(text);
                        }
                    }
                }

                if (messages.Count > 0)
                {
                    return string.Join(" ", messages);
                }
            }

            // Reached when "errors" is absent, not an object, or holds only blank entries.
            if (root.TryGetProperty("detail", out var detailElement))
            {
                var detail = detailElement.GetString();
                if (!string.IsNullOrWhiteSpace(detail))
                {
                    return detail;
                }
            }

            if (root.TryGetProperty("title", out var titleElement))
            {
                var title = titleElement.GetString();
                if (!string.IsNullOrWhiteSpace(title))
                {
                    return title;
                }
            }
        }
        catch (System.Text.Json.JsonException)
        {
        }

        // Used for bodies that are not JSON, or JSON without usable fields; for example, the
        // unparseable text  "Server error  yields Server error.
        return content.Trim().Trim('"');
    }
}

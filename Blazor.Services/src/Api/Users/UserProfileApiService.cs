/*
 * Loads and updates the current user's profile, and uploads or removes the profile image. Each
 * operation passes its pending call to ReadAsync and returns the profile the server sends back.
 * ReadAsync logs a failed status, throws through EnsureSuccessStatusCode, and throws
 * InvalidOperationException on a null body. Callers therefore get either a profile or an
 * exception.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Users;

namespace Blazor.Services.Api.Users;

/// <summary>
/// API service for the current user's own profile on the "WebAPI" client.
/// </summary>
public class UserProfileApiService : IUserProfileApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<UserProfileApiService> _logger;
    private const string BaseUrl = "api/users/profile";

    public UserProfileApiService(HttpClient httpClient, ILogger<UserProfileApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public Task<UserProfileDto> GetProfileAsync() => ReadAsync(_httpClient.GetAsync(BaseUrl), "load");

    /// <inheritdoc/>
    public Task<UserProfileDto> UpdateProfileAsync(UserProfileDto profile) => ReadAsync(_httpClient.PutAsJsonAsync(BaseUrl, profile), "update");

    /// <inheritdoc/>
    public Task<UserProfileDto> UploadProfileImageAsync(Stream stream, string fileName, string contentType)
    {
        // The image goes as a multipart form file, its content type set so the server can check it.
        var file = new StreamContent(stream);
        // A contentType string that is not a valid media type throws here, before any request is
        // sent.
        file.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        // The form field is named file and carries fileName. The stream is read while the request
        // is sent and is not disposed here, so the caller must keep it open until the returned
        // task completes.
        var form = new MultipartFormDataContent { { file, "file", fileName } };
        return ReadAsync(_httpClient.PostAsync($"{BaseUrl}/image", form), "upload image");
    }

    /// <inheritdoc/>
    public Task<UserProfileDto> RemoveProfileImageAsync() => ReadAsync(_httpClient.DeleteAsync($"{BaseUrl}/image"), "remove image");

    /// <summary>
    /// action only fills the log and exception texts; for example, a failed upload is logged as
    /// "Profile upload image failed with" and then the status.
    /// </summary>
    private async Task<UserProfileDto> ReadAsync(Task<HttpResponseMessage> call, string action)
    {
        var response = await call;
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Profile {Action} failed with {StatusCode}", action, response.StatusCode);
        }

        response.EnsureSuccessStatusCode();
        // A successful answer with a JSON null body is treated as an error, not returned as null.
        return await response.Content.ReadFromJsonAsync<UserProfileDto>()
            ?? throw new InvalidOperationException($"Profile {action} returned no profile");
    }
}

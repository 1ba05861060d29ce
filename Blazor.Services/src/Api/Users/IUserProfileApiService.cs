using Shared.Model.DTO.Users;

namespace Blazor.Services.Api.Users;

/// <summary>
/// API service for the current user's own profile.
/// </summary>
public interface IUserProfileApiService
{
    Task<UserProfileDto> GetProfileAsync();
    Task<UserProfileDto> UpdateProfileAsync(UserProfileDto profile);
    /// <summary>
    /// The content type travels with the stream so the service can validate and store the image.
    /// </summary>
    Task<UserProfileDto> UploadProfileImageAsync(Stream stream, string fileName, string contentType);
    /// <summary>
    /// Returns the updated profile with the image cleared.
    /// </summary>
    Task<UserProfileDto> RemoveProfileImageAsync();
}

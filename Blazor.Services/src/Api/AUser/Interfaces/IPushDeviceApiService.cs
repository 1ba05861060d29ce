/*
 * Declares registration and removal of push devices. Both calls return a nullable read-only list
 * of registrations and take an optional cancellation token.
 */
using Shared.Model.DTO.Notifications;

namespace Blazor.Services.Api.AUser.Interfaces;

public interface IPushDeviceApiService
{
    Task<IReadOnlyList<PushDeviceRegistrationDto>?> RegisterDeviceAsync(
        RegisterPushDeviceRequestDto request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Removal is keyed by a string device id, not a Guid.
    /// </summary>
    Task<IReadOnlyList<PushDeviceRegistrationDto>?> RemoveDeviceAsync(
        string deviceId,
        CancellationToken cancellationToken = default);
}

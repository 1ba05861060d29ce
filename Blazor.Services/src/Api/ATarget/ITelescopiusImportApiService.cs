using Shared.Model.DTO.ATarget;

namespace Blazor.Services.Api.ATarget;

/// <summary>
/// Client contract for the Telescopius target import.
/// </summary>
public interface ITelescopiusImportApiService
{
    /// <summary>
    /// Previews a Telescopius CSV without persisting anything.
    /// </summary>
    Task<List<TelescopiusImportRowDto>> PreviewAsync(string csvContent);

    /// <summary>
    /// Imports the Telescopius data described by <paramref name="request"/>.
    /// </summary>
    Task<TelescopiusImportResponseDto?> ImportAsync(TelescopiusImportRequestDto request);
}

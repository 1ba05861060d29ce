/*
 * Declares a client for NASA Astronomy Picture of the Day entries, fetched either for the last
 * three days or for one date.
 */
using Shared.Model.DTO.Nasa;

namespace Blazor.Services.Api.AImage.Interfaces;

public interface INasaApodApiService
{
    Task<List<ApodEntryDto>> GetLastThreeDaysApodAsync(CancellationToken cancellationToken = default);
    Task<ApodEntryDto?> GetApodForDateAsync(DateTime date, CancellationToken cancellationToken = default);
}

/*
 * Declares client calls to submit bug reports, list them and resolve one report by id.
 */
using Shared.Model.DTO.Users;

namespace Blazor.Services.Api.AUser.Interfaces;

public interface IBugReportApiService
{
    Task<BugReportDto?> SubmitBugReportAsync(CreateBugReportDto request);
    /// <summary>
    /// The count parameter defaults to 500.
    /// </summary>
    Task<List<BugReportDto>> GetBugReportsAsync(int count = 500);
    Task<ResolveBugReportResultDto?> ResolveBugReportAsync(Guid reportId, ResolveBugReportRequestDto request);
}

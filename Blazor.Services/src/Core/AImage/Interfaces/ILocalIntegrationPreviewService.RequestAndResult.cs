/*
 * Declares one cancellable call that builds a local integration preview from a request and
 * captured frames; the result may be null.
 */
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Core.AImage.Interfaces;

public interface ILocalIntegrationPreviewService
{
    Task<LocalIntegrationPreviewResult?> GeneratePreviewAsync(
        LocalIntegrationPreviewRequest request,
        IReadOnlyList<CapturedImageDto> frames,
        CancellationToken cancellationToken = default);
}

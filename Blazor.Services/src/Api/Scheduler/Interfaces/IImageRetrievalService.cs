using Shared.Model.Enums;

namespace Blazor.Services.Api.Scheduler.Interfaces;

/// <summary>
/// Fetches the bytes of captured images and of their server-generated previews.
/// </summary>
public interface IImageRetrievalService
{
    Task<ImageRetrievalResult> GetGeneratedImageAsync(Guid imageId, int maxPayloadBytes);
    Task<ImageRetrievalResult> GetCapturedImageAsync(Guid imageId, ImageHistoryVariant variant, int maxPayloadBytes);
}

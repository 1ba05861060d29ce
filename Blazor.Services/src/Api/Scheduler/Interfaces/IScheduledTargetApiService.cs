/*
 * Declares the client-side contract for reading, creating, updating and deleting scheduled
 * targets, all exchanged as scheduler DTOs. Lookups filter by observatory, equipment or status,
 * and several take an opt-in flag for a captured-images summary that defaults to off. It also
 * covers per-goal progress, clearing a temporary skip, and attaching, fetching or removing an
 * AstroBin image for a target.
 */
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.Scheduler.Interfaces;

public interface IScheduledTargetApiService
{
    Task<List<ScheduledTargetDto>> GetScheduledTargetsAsync(bool includeCapturedImagesSummary = false);
    Task<List<ScheduledTargetDto>> GetScheduledTargetsByObservatoryAsync(Guid observatoryId, bool includeCapturedImagesSummary = false);
    Task<List<ScheduledTargetDto>> GetScheduledTargetsByEquipmentAsync(Guid equipmentId);
    /// <summary>
    /// Unlike the other lookups this returns skip records rather than targets, and take caps how
    /// many come back, defaulting to 25.
    /// </summary>
    Task<List<ScheduledTargetTemporarySkipDto>> GetTemporarilySkippedTargetsByEquipmentAsync(Guid equipmentId, int take = 25);
    Task<List<ScheduledTargetDto>> GetScheduledTargetsByStatusAsync(string status, bool includeCapturedImagesSummary = false);
    Task<List<ScheduledTargetDto>> GetTargetsForSchedulingAsync(Guid observatoryId, Guid equipmentId);
    Task<List<ScheduledTargetDto>> GetAllTargetsForPreviewAsync(Guid observatoryId, Guid equipmentId);
    Task<ScheduledTargetDto> GetScheduledTargetByIdAsync(Guid id);
    Task<ScheduledTargetDto> CreateScheduledTargetAsync(CreateScheduledTargetDto createDto);
    Task<ScheduledTargetDto> UpdateScheduledTargetAsync(UpdateScheduledTargetDto updateDto);
    Task<ScheduledTargetDto> ClearTemporarySkipAsync(Guid id);
    Task<bool> DeleteScheduledTargetAsync(Guid id);
    Task<ImagingGoalDto> UpdateImagingGoalProgressAsync(Guid goalId, double completedMinutes);
    Task<(string ImageData, string ContentType)?> GetAstroBinCachedImageAsync(string astroBinImageId);
    Task<(bool Success, string? AstroBinImageId, string? AstroBinImageUrl)> AssignAstroBinImageAsync(Guid scheduledTargetId, string astroBinImageId);
    Task<bool> RemoveAstroBinImageAsync(Guid scheduledTargetId);
}

/*
 * Declares observation note CRUD: notes listed per deep-sky object id as a nullable collection,
 * one note by its own id, create and update from separate DTOs, and delete reporting a bool.
 */
using Shared.Model.DTO.DSO;

namespace Blazor.Services.Api.DSO.Interfaces;

public interface IObservationNoteApiService
{
    Task<IEnumerable<ObservationNoteDto>?> GetObservationNotesAsync(Guid deepSkyObjectId);
    Task<ObservationNoteDto> GetObservationNoteByIdAsync(Guid id);
    Task<ObservationNoteDto> CreateObservationNoteAsync(CreateObservationNoteDto createDto);
    Task<ObservationNoteDto> UpdateObservationNoteAsync(Guid id, UpdateObservationNoteDto updateDto);
    Task<bool> DeleteObservationNoteAsync(Guid id);
}

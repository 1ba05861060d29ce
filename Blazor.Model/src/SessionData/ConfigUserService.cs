using Shared.Model.DTO.Astro;

namespace Blazor.Model.SessionData;

/// <summary>
/// The user's planning choices held by the session: the date being observed and the observatory
/// picked last. The night of the date is loaded through the session's AstronomicalDataLoader.
/// </summary>
public class ConfigUserService
{
    private readonly SessionData _session;
    private DateTime? _dateOfObservering;

    public ConfigUserService(SessionData session)
    {
        _session = session;
    }

    /// <summary>
    /// Until a date is chosen, the date of the session's current night.
    /// </summary>
    public DateTime DateOfObservering
    {
        get => _dateOfObservering ?? _session.CurrentAstronomicalData.Date;
        set => _dateOfObservering = value;
    }

    public Guid? LastSelectedObservatoryId { get; private set; }

    public Task SaveLastSelectedObservatoryAsync(Guid observatoryId)
    {
        LastSelectedObservatoryId = observatoryId;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The night of DateOfObservering at the selected observatory. Without an observatory, a
    /// loader or an answer, a night that carries only the date (as the session starts with).
    /// </summary>
    public async Task<AstronomicalData> GetAstronomicalDataForDate()
    {
        var observatory = _session.SelectedObservatory;
        if (observatory is not null && _session.AstronomicalDataLoader is not null)
        {
            var data = await _session.AstronomicalDataLoader(observatory, DateOfObservering);
            if (data is not null)
            {
                return data;
            }
        }

        return new AstronomicalData { Date = DateOfObservering };
    }

    /// <summary>
    /// Start of astronomical darkness in the night of DateOfObservering; null when the sun does
    /// not go that low or the night cannot be loaded.
    /// </summary>
    public async Task<DateTime?> GetAstroNightStart()
        => (await GetAstronomicalDataForDate()).AstronomicalBegin;
}

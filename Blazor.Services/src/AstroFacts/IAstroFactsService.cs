namespace Blazor.Services.AstroFacts;

/// <summary>
/// Service interface for retrieving astrophotography facts
/// </summary>
public interface IAstroFactsService
{
    /// <summary>
    /// Gets a random astrophotography fact
    /// </summary>
    /// <returns>A random astro fact string</returns>
    string GetRandomFact();
    
    /// <summary>
    /// Gets the astro fact of the day (same fact throughout the day, changes daily)
    /// </summary>
    /// <returns>The astro fact for today</returns>
    string GetFactOfTheDay();
}

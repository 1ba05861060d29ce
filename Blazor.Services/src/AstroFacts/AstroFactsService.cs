/*
 * Serves short astronomy facts from a fixed in-memory list of 60 strings, with two ways to pick
 * one. A random pick uses an instance-held generator, so successive calls can return different
 * facts, including repeats. The daily pick ignores that generator and is derived only from the
 * current UTC date, so every call on the same UTC day returns the same fact. Both methods read the
 * same static array, and neither changes any state except the generator's.
 */
namespace Blazor.Services.AstroFacts;

/// <summary>
/// Implements IAstroFactsService by picking an entry from the shared Facts array; every returned
/// string is one of its entries.
/// </summary>
public class AstroFactsService : IAstroFactsService
{
    /// <summary>
    /// One generator per service instance, created once and reused, so its sequence carries on
    /// across calls instead of being reseeded each time.
    /// </summary>
    private readonly Random _random = new();

    public string GetRandomFact()
    {
        // Random.Next(n) returns 0 to n-1, so with 60 facts the index stays in 0..59 and every
        // fact can be chosen. Repeats are possible, even on back-to-back calls.
        return Facts[_random.Next(Facts.Length)];
    }

    /// <summary>
    /// Returns a date-based fact, so callers get the same text all day on the same UTC date without
    /// storing anything.
    /// </summary>
    public string GetFactOfTheDay()
    {
        //just advance one by each day of the year
        var factNumber = (DateTime.UtcNow.DayOfYear % Facts.Length);
        // DayOfYear runs 1 to 365, or 366 in a leap year, and the modulo keeps the index inside
        // the array. For example, day 75 gives 75 % 60 = 15, and day 60 gives index 0. The cycle
        // restarts unevenly at New Year: day 365 gives index 5, then January 1 gives index 1.
        // Because UtcNow is used, the fact changes at UTC midnight, not at local midnight.
        return Facts[factNumber];
    }

    /// <summary>
    /// Static and shared by all instances, and both methods index it by its Length. Adding or
    /// removing entries therefore changes which fact a given day maps to. An empty array would make
    /// both methods throw.
    /// </summary>
    private static readonly string[] Facts =
    [
        "The Sun accounts for 99.86% of the mass in our solar system.",
        "A day on Venus is longer than a year on Venus.",
        "Neutron stars are so dense that a teaspoon would weigh about 6 billion tons.",
        "The Milky Way galaxy is on a collision course with Andromeda, expected in about 4.5 billion years.",
        "Light from the Sun takes about 8 minutes and 20 seconds to reach Earth.",
        "There are more stars in the universe than grains of sand on all of Earth's beaches.",
        "The Hubble Space Telescope can see galaxies 13.4 billion light-years away.",
        "Saturn would float if you could find a bathtub big enough, as its density is less than water.",
        "A full NASA spacesuit costs approximately $12 million.",
        "The footprints on the Moon will likely stay there for 100 million years.",
        "One million Earths could fit inside the Sun.",
        "The largest known star, UY Scuti, has a radius about 1,700 times larger than the Sun.",
        "Black holes can spin at nearly the speed of light.",
        "The Olympus Mons volcano on Mars is nearly three times the height of Mount Everest.",
        "Jupiter's Great Red Spot is a storm that has been raging for at least 400 years.",
        "The Voyager 1 spacecraft is the most distant human-made object from Earth.",
        "A pulsar can rotate up to 716 times per second.",
        "The coldest place in the universe is the Boomerang Nebula at -272°C.",
        "Gamma-ray bursts release more energy in 10 seconds than the Sun will in its entire lifetime.",
        "The Orion Nebula is visible to the naked eye and is a stellar nursery.",
        "Betelgeuse is so large that if it replaced the Sun, it would engulf Mars.",
        "The cosmic microwave background radiation is the afterglow of the Big Bang.",
        "There are approximately 100-400 billion stars in our Milky Way galaxy.",
        "The nearest star to Earth (after the Sun) is Proxima Centauri, 4.24 light-years away.",
        "A year on Mercury is only 88 Earth days.",
        "The rings of Saturn are mostly made of ice particles with some rocky debris.",
        "Io, Jupiter's moon, is the most volcanically active body in the solar system.",
        "The Andromeda Galaxy is approaching us at about 110 km per second.",
        "Quasars are the brightest objects in the universe, powered by supermassive black holes.",
        "The observable universe contains about 2 trillion galaxies.",
        "Pluto's largest moon, Charon, is so big that Pluto and Charon orbit each other.",
        "The Sun loses about 4 million tons of mass every second through nuclear fusion.",
        "Mars has the largest dust storms in the solar system, lasting for months.",
        "A photon takes about 100,000 years to travel from the Sun's core to its surface.",
        "The Crab Nebula is the remnant of a supernova observed by Chinese astronomers in 1054 AD.",
        "Europa, Jupiter's moon, likely has more water than all of Earth's oceans combined.",
        "The magnetic field of a magnetar is about a trillion times stronger than Earth's.",
        "The farthest galaxy ever observed is GN-z11, 13.4 billion light-years away.",
        "Titan, Saturn's moon, has lakes and rivers of liquid methane and ethane.",
        "The Horsehead Nebula in Orion is about 1,500 light-years from Earth.",
        "Sirius, the brightest star in the night sky, is actually a binary star system.",
        "The ISS orbits Earth at about 28,000 km/h, completing an orbit every 90 minutes.",
        "The Pillars of Creation in the Eagle Nebula are about 5 light-years tall.",
        "Sagittarius A*, the black hole at the center of our galaxy, has 4 million solar masses.",
        "The asteroid belt contains millions of objects but only accounts for 4% of the Moon's mass.",
        "Polaris, the North Star, is actually a triple star system.",
        "The Whirlpool Galaxy was the first to be classified as a spiral galaxy.",
        "A magnetar's starquake can release more energy than the Sun does in 250,000 years.",
        "The Kuiper Belt extends from Neptune's orbit to about 50 AU from the Sun.",
        "Dark energy makes up about 68% of the universe, yet we don't know what it is.",
        "The James Webb Space Telescope orbits the Sun at Lagrange Point 2, 1.5 million km from Earth.",
        "Vega was the first star (other than the Sun) to be photographed in 1850.",
        "The Tarantula Nebula is the most active star-forming region in the Local Group.",
        "Binary stars are more common than single stars like our Sun.",
        "The helix Nebula, also known as the 'Eye of God', is about 700 light-years away.",
        "Supernova explosions create elements heavier than iron, including gold and platinum.",
        "The Oort Cloud is thought to extend up to 2 light-years from the Sun.",
        "M87's black hole was the first ever to be directly imaged in 2019.",
        "Red dwarf stars can burn for trillions of years, far longer than the current age of the universe.",
        "The Triangulum Galaxy is the third-largest in our Local Group after Andromeda and the Milky Way."
    ];
}

using Microsoft.Extensions.DependencyInjection;

namespace Blazor.Services.Core.Astrometry
{
    /// <summary>
    /// Registers the astrometry services of the hosts.
    /// </summary>
    public static class AstrometryServiceFactory
    {
        /// <summary>
        /// Adds the astrometry services. The astrometry analysis here is an abstract base
        /// (<see cref="BaseAstrometryService"/>) with no concrete solver yet, and no component asks
        /// for one, so nothing is added; the hosts' call stays in place for when one exists.
        /// </summary>
        public static IServiceCollection AddAstrometryServices(this IServiceCollection services)
        {
            ArgumentNullException.ThrowIfNull(services);
            return services;
        }
    }
}

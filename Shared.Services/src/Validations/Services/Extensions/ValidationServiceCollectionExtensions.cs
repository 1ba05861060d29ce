using FluentValidation;
using Microsoft.Extensions.DependencyInjection;

namespace Shared.Services.Validations.Services.Extensions;

/// <summary>
/// Registration of the shared validators.
/// </summary>
public static class ValidationServiceCollectionExtensions
{
    /// <summary>
    /// Registers every validator of this assembly as IValidator&lt;T&gt; for the type it validates.
    /// </summary>
    public static IServiceCollection AddSharedValidationServices(this IServiceCollection services)
    {
        services.AddValidatorsFromAssemblyContaining(typeof(ValidationServiceCollectionExtensions), ServiceLifetime.Scoped);
        return services;
    }
}

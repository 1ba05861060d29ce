/*
 * Makes the same overload choice as the execution service but synchronously. It builds a new
 * service, with a fresh astronomy service and null loggers, on every call.
 */
using System.Collections.Generic;
using Blazor.UI.RCL.Services.Interfaces;
using Shared.Services.Astronomy;
using Shared.Services.Astronomy.Interfaces;
using Microsoft.Extensions.Logging.Abstractions;

namespace Blazor.UI.RCL.Services {
    public static class ImagingPossibilitiesExecutionStatic {
        public static List<DailyImagingPossibility> CalculateExactStatic(
            ImagingPossibilitiesCalculationRequest request) {
            var service = new ImagingPossibilitiesService(new AASharpAstronomyService(NullLogger<AASharpAstronomyService>.Instance), NullLogger<ImagingPossibilitiesService>.Instance);
            // Named assignments are used only when the list is non-null and has at least one
            // entry. GetAwaiter().GetResult() blocks the calling thread until the result is ready
            // and surfaces exceptions unwrapped rather than as AggregateException.
            return request.NamedFilterAssignments?.Count is > 0
                ? service.CalculateImagingPossibilitiesAsync(
                    request.Dso,
                    request.Observatory,
                    request.StartDate,
                    request.EndDate,
                    request.NamedFilterAssignments).GetAwaiter().GetResult()
                : service.CalculateImagingPossibilitiesAsync(
                    request.Dso,
                    request.Observatory,
                    request.StartDate,
                    request.EndDate,
                    request.FilterAssignments,
                    request.MoonAvoidanceProfiles).GetAwaiter().GetResult();
        }
    }
}

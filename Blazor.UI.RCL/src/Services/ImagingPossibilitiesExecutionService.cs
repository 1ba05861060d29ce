/*
 * Runs an imaging-possibilities calculation on a thread-pool thread and returns its daily results.
 * It chooses the service overload by which filter data the request carries.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Blazor.UI.RCL.Services.Interfaces;
using Shared.Services.Astronomy;

namespace Blazor.UI.RCL.Services {
    public sealed class ImagingPossibilitiesExecutionService : IImagingPossibilitiesExecutionService {
        private readonly IImagingPossibilitiesService _imagingPossibilitiesService;

        public ImagingPossibilitiesExecutionService(IImagingPossibilitiesService imagingPossibilitiesService) {
            _imagingPossibilitiesService = imagingPossibilitiesService;
        }

        public async Task<List<DailyImagingPossibility>> CalculateAsync(ImagingPossibilitiesCalculationRequest request, CancellationToken cancellationToken = default) {
            // Cancellation is checked before queueing, when the work starts and after it ends. The
            // token is not passed to the calculation itself, so a cancel during it is noticed only
            // once it returns.
            cancellationToken.ThrowIfCancellationRequested();

            return await Task.Run(async () => {
                cancellationToken.ThrowIfCancellationRequested();

                // ConfigureAwait(false) lets the continuation run without returning to the
                // caller's context.
                var possibilities = await CalculateExactAsync(request).ConfigureAwait(false);

                cancellationToken.ThrowIfCancellationRequested();
                return possibilities;
            }, cancellationToken).ConfigureAwait(false);
        }

        private Task<List<DailyImagingPossibility>> CalculateExactAsync(ImagingPossibilitiesCalculationRequest request) {
            // Named filter assignments win when present and non-empty, and a null list counts as
            // empty. Otherwise the plain assignments are used together with the moon avoidance
            // profiles.
            if (request.NamedFilterAssignments?.Count is > 0) {
                return _imagingPossibilitiesService.CalculateImagingPossibilitiesAsync(
                    request.Dso,
                    request.Observatory,
                    request.StartDate,
                    request.EndDate,
                    request.NamedFilterAssignments);
            }

            return _imagingPossibilitiesService.CalculateImagingPossibilitiesAsync(
                request.Dso,
                request.Observatory,
                request.StartDate,
                request.EndDate,
                request.FilterAssignments,
                request.MoonAvoidanceProfiles);
        }
    }
}

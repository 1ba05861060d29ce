/*
 * Decides whether a guider is shown as connected: either the connected flag is true or there is
 * telemetry, meaning IsGuiding is true or any of the three RMS values is present. The
 * ClientStatusDto overloads return false for a null client and otherwise pass on its guiding
 * fields.
 */
using Shared.Model.DTO.Client;

namespace Blazor.UI.RCL.Helpers;

public static class GuiderStatusHelper
{
    public static bool IsEffectivelyConnected(
        bool? isConnected,
        bool? isGuiding,
        double? totalRms,
        double? raRms = null,
        double? decRms = null)
        => isConnected == true || HasTelemetry(isGuiding, totalRms, raRms, decRms);

    public static bool HasTelemetry(
        bool? isGuiding,
        double? totalRms,
        double? raRms = null,
        double? decRms = null)
        => isGuiding == true || totalRms.HasValue || raRms.HasValue || decRms.HasValue;

    public static bool IsEffectivelyConnected(ClientStatusDto? client)
        => client is not null && IsEffectivelyConnected(
            client.IsGuiderConnected,
            client.IsGuiding,
            client.GuidingRmsArcsec,
            client.GuidingRaRms,
            client.GuidingDecRms);

    public static bool HasTelemetry(ClientStatusDto? client)
        => client is not null && HasTelemetry(
            client.IsGuiding,
            client.GuidingRmsArcsec,
            client.GuidingRaRms,
            client.GuidingDecRms);
}

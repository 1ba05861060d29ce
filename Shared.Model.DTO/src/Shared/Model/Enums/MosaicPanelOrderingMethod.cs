/*
 * Ways to order mosaic panels: automatically by observability, manually, by shooting order, or by
 * another named scheme.
 */
namespace Shared.Model.Enums;

public enum MosaicPanelOrderingMethod
{
    AutoMaxObservabilityFirst,
    AutoMinObservabilityFirst,
    AutoOptimizeMaxObs,
    AutoOptimizeMinObs,
    Manual,
    ShootingOrder,
    SkyArrowsQuickmosaic
}

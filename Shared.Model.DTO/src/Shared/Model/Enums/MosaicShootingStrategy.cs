/*
 * How mosaic panels are shot: in parallel or sequentially.
 */
namespace Shared.Model.Enums;

public enum MosaicShootingStrategy
{
    Parallel,
    Sequential,
    SequentialPanels
}

/*
 * When a safety rule applies: at all times, or relative to twilight.
 */
namespace Shared.Model.DTO.Settings;

public enum RuntimeSafetyActivationType
{
    Always,
    RelativeTwilight
}

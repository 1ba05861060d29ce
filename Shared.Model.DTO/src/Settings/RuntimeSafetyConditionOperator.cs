/*
 * Comparison that a safety condition uses: equality or greater than.
 */
namespace Shared.Model.DTO.Settings;

public enum RuntimeSafetyConditionOperator
{
    Equal,
    GreaterThan
}

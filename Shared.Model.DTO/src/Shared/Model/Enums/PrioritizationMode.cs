/*
 * Prioritization modes, ranging from simple priority to weighted schemes.
 */
namespace Shared.Model.Enums;

public enum PrioritizationMode
{
    AdvancedWeighted,
    AfterEvaluation,
    Simple,
    UsePriority,
    Weight,
    Weighted,
    WeightedCriteria
}

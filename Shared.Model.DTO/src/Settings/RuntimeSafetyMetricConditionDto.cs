/*
 * One condition that compares a metric, named by key, against a boolean or numeric value.
 */
namespace Shared.Model.DTO.Settings;

public class RuntimeSafetyMetricConditionDto
{
    public bool BoolValue { get; set; }
    public RuntimeSafetyConditionOperator ConditionOperator { get; set; }
    public string MetricKey { get; set; } = string.Empty;
    public double NumericValue { get; set; }
}

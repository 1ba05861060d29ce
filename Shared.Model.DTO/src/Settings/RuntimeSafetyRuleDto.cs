/*
 * A runtime safety rule. It holds one metric comparison directly (MetricKey, ConditionOperator,
 * BoolValue, NumericValue) alongside a list of Conditions. Its actions appear both as plain values
 * and as configured actions. Timing comes from the activation type, twilight reference, time
 * offset, trigger and recovery delays, cooldown and an optional nightly execution limit.
 */
namespace Shared.Model.DTO.Settings;

public class RuntimeSafetyRuleDto
{
    public List<RuntimeSafetyActionConfigDto> ActionConfigs { get; set; } = new();
    public List<SchedulerViolationAction> Actions { get; set; } = new();
    public RuntimeSafetyActivationType ActivationType { get; set; }
    public bool BoolValue { get; set; }
    public RuntimeSafetyConditionOperator ConditionOperator { get; set; }
    public List<RuntimeSafetyMetricConditionDto> Conditions { get; set; } = new();
    public int CooldownMinutes { get; set; }
    public Guid Id { get; set; }
    public bool IsEnabled { get; set; }
    public DateTime? LocalTime { get; set; }
    public int? MaxExecutionsPerNight { get; set; }
    public string? MetricKey { get; set; }
    public string? Name { get; set; }
    public string? Notes { get; set; }
    public double NumericValue { get; set; }
    public int RecoveryDelayMinutes { get; set; }
    public int TimeOffsetMinutes { get; set; }
    public int TriggerDelayMinutes { get; set; }
    public RuntimeSafetyTwilightReference TwilightReference { get; set; }
    public RuntimeSafetyUnknownDataBehavior UnknownDataBehavior { get; set; }
}

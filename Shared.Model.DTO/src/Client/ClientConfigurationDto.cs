/*
 * Per-licence client settings: automatic session start, cloud upload deferral, heartbeat interval,
 * meridian flip limits, and scheduler and safety-policy links. DefaultSchedulerConfigurationId,
 * ImagingSoftware and RuntimeStopSafetyPolicyId are the only nullable fields. Every other Guid
 * here is a plain value, so an unset one reads Guid.Empty.
 */
namespace Shared.Model.DTO.Client;

public class ClientConfigurationDto
{
    public bool AutoStartSessions { get; set; }
    public Guid ClientLicenseId { get; set; }
    public Guid? DefaultSchedulerConfigurationId { get; set; }
    public bool DeferCloudOriginalUploadsUntilAfterAstronomicalDawn { get; set; }
    public int DeferredCloudUploadOffsetMinutes { get; set; }
    public bool EnableCloudCaptureUploads { get; set; }
    public Guid EquipmentId { get; set; }
    public int HeartbeatIntervalSeconds { get; set; }
    public Guid Id { get; set; }
    public string? ImagingSoftware { get; set; }
    public bool MeridianFlipEnabled { get; set; }
    public double MeridianFlipMaxMinutesToMeridian { get; set; }
    public double MeridianFlipMinutesAfterMeridian { get; set; }
    public double MeridianFlipPauseMinutes { get; set; }
    public Guid ObservatoryId { get; set; }
    public Guid? RuntimeStopSafetyPolicyId { get; set; }
}

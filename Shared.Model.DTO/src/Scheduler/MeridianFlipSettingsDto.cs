/*
 * An on/off switch and three minute values for meridian flip timing.
 */
namespace Shared.Model.DTO.Scheduler;

public class MeridianFlipSettingsDto
{
    public bool Enabled { get; set; }
    public double MaxMinutesToMeridian { get; set; }
    public double MinutesAfterMeridian { get; set; }
    public double PauseTimeBeforeFlipMinutes { get; set; }
}

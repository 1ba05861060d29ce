namespace Shared.Model.DTO.Scheduler;

public class ImageGradeThresholds
{

}

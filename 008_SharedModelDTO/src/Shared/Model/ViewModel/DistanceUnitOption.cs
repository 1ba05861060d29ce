namespace Shared.Model.ViewModel;

public class DistanceUnitOption
{

}

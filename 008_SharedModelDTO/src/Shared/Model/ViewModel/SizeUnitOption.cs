namespace Shared.Model.ViewModel;

public class SizeUnitOption
{

}

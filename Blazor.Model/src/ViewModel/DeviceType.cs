/*
 * Device classes the client distinguishes: Desktop is 0, Mobile is 1.
 */
namespace Blazor.Model.ViewModel;

public enum DeviceType
{
    Desktop = 0,
    Mobile = 1
}

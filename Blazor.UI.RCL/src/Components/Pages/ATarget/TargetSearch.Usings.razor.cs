using Blazor.Model.ViewModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Settings;
using Shared.Model.Enums;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Schedule;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Json;
using System.Web;

namespace Blazor.UI.RCL.Components.Pages.ATarget
{
    public partial class TargetSearch : ApplicationComponentBase
    {
    }
}

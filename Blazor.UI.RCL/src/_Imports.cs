global using Microsoft.AspNetCore.Components;
global using Microsoft.AspNetCore.Components.Forms;
global using Microsoft.AspNetCore.Components.Web;
global using Microsoft.AspNetCore.Components.Routing;

global using Syncfusion.Blazor;
global using Syncfusion.Blazor.Buttons;
global using Syncfusion.Blazor.Calendars;
global using Syncfusion.Blazor.Inputs;
global using Syncfusion.Blazor.Notifications;
global using Syncfusion.Blazor.Popups;
global using Syncfusion.Blazor.Navigations;

global using Shared.Services;
global using Shared.Model;
global using Blazor.Services;
global using Blazor.Model;
global using System;
global using System.Collections.Generic;
global using System.Linq;
global using System.Net.Http;
global using System.Text;
global using System.Threading.Tasks;
